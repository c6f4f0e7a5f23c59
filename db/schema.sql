-- Tables read and written by src/Program.cs, with only the columns its SQL names.
CREATE TABLE ate_cita (cita_id int, consultorio_id int, servicio_id int, especial_id int, citado_id int, citado_nombres text, citado_apepaterno text, citado_apematerno text, resc_id int, pac_id int, cita_estado text);
CREATE TABLE ate_citado (cita_id int, consul_id int, citado_id int, serv_id int, citado_moviltelf text, citado_fec date, citado_mensaje int DEFAULT 0);
CREATE TABLE reservas_consulta (resc_id int, recu_id int);
CREATE TABLE reservas_recurso (recu_id int, rest_id int);
CREATE TABLE reservas_estacion (rest_id int);
CREATE TABLE reservas_plantilla (rest_id int, cons_id int);
CREATE TABLE consul_consultorio (cons_id int);
CREATE TABLE sales_paciente (pac_id int, users_id int, prod_id int);
CREATE TABLE sales_product (prod_id int, ptramite_official_id int);
CREATE TABLE users (id int, id_patient int);
CREATE TABLE caja_solicitud (csoli_numservicio int, espe_id int, pac_id int, csoli_estado text, radm_uso text, csoli_fecsolicitud timestamp);
CREATE TABLE res_especialidad (espe_id int, especialidad text);
CREATE TABLE sales_especialidad (espe_id int, espe_nombre text);
CREATE TABLE ate_respuesta_sms (cita_id int, citado_id int, sms_exitoso boolean, sms_fecha_registro timestamp, sms_numero_id int);
